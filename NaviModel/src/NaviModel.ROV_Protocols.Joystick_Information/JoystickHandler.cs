/*
 * Turns raw gamepad input into vehicle actions and a scaled GamepadState. Button events pass
 * through the button bindings, where the shift action toggles a second layer. Analog events pass
 * through the axis bindings, then direction and gain, before they reach the controllers.
 * Subclasses fill the bindings in the base constructor and handle actions and sliders. A setup
 * view switches the handler into button- or axis-binding mode, where input is used to rebind
 * instead of driving the vehicle. Connect must be called before any input arrives.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EJoystick.Gamepad;
using EJoystick.Gamepad.Event_Arguments;

namespace NaviModel.ROV_Protocols.Joystick_Information
{
    /// <summary>
    /// Reads the gamepad for a vehicle: button presses become the vehicle's actions (through the
    /// button bindings, with a shift layer), stick moves become a GamepadState (bound axis x
    /// direction x gain) for the controllers. Vehicles fill the bindings and react to actions;
    /// the joystick setup view rebinds buttons and axes through the binding modes.
    /// </summary>
    internal abstract class JoystickHandler : INotifyPropertyChanged
    {
        /// <summary>
        /// The flag is true when the tilt button is pressed and false when it is released.
        /// </summary>
        public delegate void CameraTiltHandler(bool startTilt);
        public delegate void GamepadStateHandler(GamepadState state);

        /// <summary>Raised when a vehicle's handler has been created and filled.</summary>
        public static event EventHandler OnLoad;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler OnConnectionChange;
        public event CameraTiltHandler OnCameraTiltUp;
        public event CameraTiltHandler OnCameraTiltDown;
        public event GamepadStateHandler OnGamepadStateChanged;

        /// <summary>
        /// These binding objects are get-only and created once, so a view can hold references to
        /// them and Reset calls change them in place.
        /// </summary>
        public JoystickButtonHandler JoystickButtonHandler { get; } = new JoystickButtonHandler();
        public JoystickAxisHandler JoystickAxisHandler { get; } = new JoystickAxisHandler();
        public JoystickDirection JoystickDirection { get; } = new JoystickDirection();
        public JoystickGain JoystickGain { get; } = new JoystickGain();
        /// <summary>Latest scaled value of every axis.</summary>
        public Dictionary<JoystickAxis, double> JoystickValues { get; } = new Dictionary<JoystickAxis, double>();

        public bool UIButtonMode { get; private set; }
        /// <summary>
        /// A null action together with a true shift flag means the next button pressed becomes the
        /// shift button.
        /// </summary>
        public int? RebindableAction { get; private set; }
        public bool? RebindablShift { get; private set; }
        public bool UIAxisMode { get; private set; }
        public JoystickAxis RebindingJoystickAxis { get; private set; }
        /// <summary>Largest stick deflection seen while an axis is being bound.</summary>
        public double HighestValue { get; private set; }
        /// <summary>
        /// Unbound means no stick has moved since axis binding started.
        /// </summary>
        private GamepadAnalogStick.AxisType highestAxis = GamepadAnalogStick.AxisType.Unbound;

        private EGamepad gamepad;
        /// <summary>
        /// False until Connect has created the gamepad.
        /// </summary>
        public bool Connected => gamepad != null && gamepad.Connected;
        public string JoystickName => gamepad?.Name;

        protected JoystickHandler()
        {
            // Every axis is seeded with 0, so JoystickValues has all keys before the first analog
            // update.
            foreach (JoystickAxis axis in Enum.GetValues(typeof(JoystickAxis)))
                JoystickValues[axis] = 0;
            // These virtual calls run subclass overrides from the base constructor, before the
            // subclass constructor body has run, so an override can use only state that already
            // exists at that point.
            PopulateButtonActionList();
            PopulateAxisList();
            // The static OnLoad fires after the bindings are filled, with the new handler as
            // sender.
            OnLoad?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Hands the handler vehicle state it works on (by key, e.g. the Defender's "light_state");
        /// a handler that needs none ignores it.
        /// </summary>
        public virtual void InitializeSpecifics(Dictionary<string, object> specifics) { }

        protected virtual void PopulateButtonActionList() { }
        /// <summary>The gamepad layout the vehicles build on (they add pitch and roll): sticks for yaw, surge, sway, heave.</summary>
        protected virtual void PopulateAxisList()
        {
            JoystickAxisHandler.Add(JoystickAxis.Yaw, GamepadAnalogStick.AxisType.X_ROTATION);
            JoystickAxisHandler.Add(JoystickAxis.Surge, GamepadAnalogStick.AxisType.Y);
            JoystickAxisHandler.Add(JoystickAxis.Sway, GamepadAnalogStick.AxisType.X);
            JoystickAxisHandler.Add(JoystickAxis.Heave, GamepadAnalogStick.AxisType.Y_ROTATION);
        }
        protected abstract void ButtonPressed(Action action);
        protected abstract void ButtonReleased(Action action);
        protected abstract void Joystick_OnSliderUpdated(object sender, SliderEventArgs args);

        public void Connect()
        {
            // A second Connect returns at once, so the gamepad handlers are never attached twice.
            if (gamepad != null)
                return;
            gamepad = new EGamepad();
            gamepad.OnButtonPressed += Gamepad_OnButtonPressed;
            gamepad.OnButtonReleased += Gamepad_OnButtonReleased;
            gamepad.OnAnalogUpdated += Gamepad_OnAnalogUpdated;
            gamepad.OnSliderUpdated += Joystick_OnSliderUpdated;
            // The gamepad's connection change is raised again with this handler as sender.
            gamepad.OnConnectionChanged += (s, e) => OnConnectionChange?.Invoke(this, EventArgs.Empty);
            gamepad.Initialize();
        }

        #region Input

        private void Gamepad_OnButtonPressed(object sender, ButtonPressEventArgs args)
        {
            // In binding mode the press only selects the button to bind; the vehicle does not see
            // it.
            if (UIButtonMode)
            {
                BindButton(args.Button);
                return;
            }
            Action action = JoystickButtonHandler.GetAction(args.Button);
            // Shift toggles on each press rather than while held, and it is never passed on to the
            // vehicle.
            if (action == Action.Shift)
            {
                JoystickButtonHandler.FlipShiftState();
                return;
            }
            // The tilt events fire first, and the tilt action is still passed on to ButtonPressed.
            if (action == Action.CameraTiltUp) OnCameraTiltUp?.Invoke(true);
            if (action == Action.CameraTiltDown) OnCameraTiltDown?.Invoke(true);
            ButtonPressed(action);
        }

        private void Gamepad_OnButtonReleased(object sender, ButtonPressEventArgs args)
        {
            // Because BindButton ends binding mode on the press, the release of that same button
            // arrives outside binding mode and goes to ButtonReleased under its newly bound
            // action.
            if (UIButtonMode)
                return;
            Action action = JoystickButtonHandler.GetAction(args.Button);
            if (action == Action.CameraTiltUp) OnCameraTiltUp?.Invoke(false);
            if (action == Action.CameraTiltDown) OnCameraTiltDown?.Invoke(false);
            ButtonReleased(action);
        }

        private void Gamepad_OnAnalogUpdated(object sender, AnalogEventArgs args)
        {
            // While an axis is being bound, no state is published and JoystickValues keep their
            // last values.
            if (UIAxisMode)
            {
                TrackAxisForBinding(args.AnalogState);
                return;
            }
            var values = new Dictionary<JoystickAxis, double>();
            foreach (JoystickAxis axis in Enum.GetValues(typeof(JoystickAxis)))
            {
                // The bound value is negated when the axis is reversed and then multiplied by its
                // gain; for example, 0.5 on a reversed axis with gain 2 gives -1.0.
                JoystickAxisHandler.GetAxisValue(args.AnalogState, axis, out double value);
                // An axis missing from the direction table is treated as not reversed.
                bool reversed = JoystickDirection.GetDirections.TryGetValue(axis, out bool r) && r;
                values[axis] = (reversed ? -value : value) * JoystickGain.Get(axis);
                JoystickValues[axis] = values[axis];
            }
            // Without a gamepad, the range falls back to 1000.
            OnGamepadStateChanged?.Invoke(new GamepadState(values, JoystickGain, gamepad?.Range ?? 1000));
        }

        #endregion

        #region Rebinding

        /// <summary>
        /// The next button pressed is bound to the action (or, with a null action and shift, becomes
        /// the shift button).
        /// </summary>
        public void SetActionInputButton(int? action, bool shift = false)
        {
            // All binding fields are set before the notification, but only UIButtonMode is
            // announced.
            UIButtonMode = true;
            RebindableAction = action;
            RebindablShift = shift;
            OnPropertyChanged(nameof(UIButtonMode));
        }

        public void StopButtonBinding()
        {
            UIButtonMode = false;
            RebindableAction = null;
            RebindablShift = null;
            OnPropertyChanged(nameof(UIButtonMode));
        }

        private void BindButton(GamepadButton button)
        {
            // With no action and no shift flag, nothing is bound, but binding mode still ends.
            if (RebindableAction == null)
            {
                if (RebindablShift == true)
                    JoystickButtonHandler.ChangeShiftButton(button);
            }
            else
                JoystickButtonHandler.BindToAction(RebindableAction.Value, button, RebindablShift == true);
            StopButtonBinding();
        }

        /// <summary>The stick moved furthest until StopAxisBinding is bound to the axis.</summary>
        public void SetAxisbindingMode(JoystickAxis axis)
        {
            // Clearing the maximum and the axis keeps an earlier binding session from carrying
            // over.
            UIAxisMode = true;
            RebindingJoystickAxis = axis;
            HighestValue = 0;
            highestAxis = GamepadAnalogStick.AxisType.Unbound;
            OnPropertyChanged(nameof(UIAxisMode));
        }

        public void StopAxisBinding()
        {
            // If no stick moved during the session, the existing axis binding stays unchanged.
            if (UIAxisMode && highestAxis != GamepadAnalogStick.AxisType.Unbound)
                JoystickAxisHandler.RebindAxis(RebindingJoystickAxis, highestAxis);
            UIAxisMode = false;
            OnPropertyChanged(nameof(UIAxisMode));
        }

        private void TrackAxisForBinding(EJoystick.Gamepad.State_Information.AnalogState state)
        {
            var candidates = new[]
            {
                (GamepadAnalogStick.AxisType.X, state.AxisState.X),
                (GamepadAnalogStick.AxisType.Y, state.AxisState.Y),
                (GamepadAnalogStick.AxisType.Z, state.AxisState.Z),
                (GamepadAnalogStick.AxisType.X_ROTATION, state.RotationState.XRotation),
                (GamepadAnalogStick.AxisType.Y_ROTATION, state.RotationState.YRotation),
                (GamepadAnalogStick.AxisType.Z_ROTATION, state.RotationState.ZRotation),
            };
            // The candidate with the largest absolute value wins; because OrderByDescending is
            // stable, a tie goes to the earlier entry. For example, X=-800 and Y=300 picks X with
            // 800.
            var best = candidates.OrderByDescending(c => Math.Abs(c.Item2)).First();
            // Only a strictly larger deflection replaces the current one, so HighestValue only
            // grows during a session.
            if (Math.Abs(best.Item2) > HighestValue)
            {
                HighestValue = Math.Abs(best.Item2);
                highestAxis = best.Item1;
                OnPropertyChanged(nameof(HighestValue));
            }
        }

        public void ResetButtons()
        {
            JoystickButtonHandler.SetToDefault();
            OnPropertyChanged(nameof(JoystickButtonHandler));
        }

        public void ResetAxis()
        {
            JoystickAxisHandler.SetToDefault();
            OnPropertyChanged(nameof(JoystickAxisHandler));
        }

        #endregion

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
