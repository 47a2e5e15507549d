/*
 * Keeps the gamepad's analog axes and button bindings for a derived handler. The constructor first
 * builds the degree-of-freedom-to-axis map through the abstract CreateAxisControls and copies it
 * as the defaults, and only then creates the EGamepad device and attaches the six event handlers.
 * Analog events reach the derived class, which reads values through TryGetAxisValue and writes
 * them into AxisValues, indexed by DegreeOfFreedom. RegisterButtonClick fills two dictionaries
 * that the derived class reads to run actions on press and release. Serialize stores and restores
 * only the axis map, as strings that join the degree of freedom and the axis.
 */
using EJoystick.Gamepad;
using EJoystick.Gamepad.Event_Arguments;
using Alvetro.Common.ESerializer;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.KudaCore
{
    internal abstract class BaseGamepadHandler
    {
        /// <summary>
        /// Matches the six DegreeOfFreedom members, so AxisValues has one slot per member at index
        /// (int)member, from Roll = 0 to Heave = 5.
        /// </summary>
        private const int AmountOfAxes = 6;

        protected enum DegreeOfFreedom
        {
            Roll,
            Pitch,
            Yaw,
            Surge,
            Sway,
            Heave
        }

        public bool Connected { get; private set; }

        /// <summary>
        /// Bindings used at run time, keyed by button. They are looked up by uniqueActionId when a
        /// registration is repeated.
        /// </summary>
        protected ConcurrentDictionary<GamepadButton, GamepadAction> currentButtonActions = new ConcurrentDictionary<GamepadButton, GamepadAction>();
        /// <summary>
        /// Last action registered for each button. A later registration on the same button replaces
        /// the earlier one here, even when the current map keeps both.
        /// </summary>
        protected ConcurrentDictionary<GamepadButton, GamepadAction> defaultButtonActions = new ConcurrentDictionary<GamepadButton, GamepadAction>();
        /// <summary>
        /// Starts at all zeros. A slot that the derived class never writes stays 0.
        /// </summary>
        public double[] AxisValues { get; private set; } = new double[AmountOfAxes];

        /// <summary>
        /// Axis map read by TryGetAxisValue. Loading replaces the whole dictionary, and
        /// defaultAxisControls keeps the map that CreateAxisControls built.
        /// </summary>
        private ConcurrentDictionary<DegreeOfFreedom, GamepadAnalogStick.AxisType> currentAxisControls = new ConcurrentDictionary<DegreeOfFreedom, GamepadAnalogStick.AxisType>();
        private ConcurrentDictionary<DegreeOfFreedom, GamepadAnalogStick.AxisType> defaultAxisControls = new ConcurrentDictionary<DegreeOfFreedom, GamepadAnalogStick.AxisType>();

        private EGamepad gamepad;

        /// <summary>
        /// The axis map must exist before Initialize subscribes to events, because an analog event
        /// would otherwise find no mapping. CreateAxisControls runs during base construction, so
        /// overrides must not depend on fields that a derived constructor sets.
        /// </summary>
        public BaseGamepadHandler()
        {
            InitializeAxisControls();
            Initialize();
        }

        private void InitializeAxisControls()
        {
            currentAxisControls = CreateAxisControls();
            // Copies the entries, so a later change to the current map leaves the defaults
            // unchanged.
            defaultAxisControls = new ConcurrentDictionary<DegreeOfFreedom, GamepadAnalogStick.AxisType>(currentAxisControls);
        }
        protected abstract ConcurrentDictionary<DegreeOfFreedom, GamepadAnalogStick.AxisType> CreateAxisControls();

        /// <summary>
        /// Can be called again, as Connect does. Each call disposes and detaches the previous
        /// device before it creates a new one. Any exception is caught and nothing is reported, so
        /// a failed call can leave gamepad null, or set but without event handlers attached.
        /// </summary>
        public void Initialize()
        {
            try
            {
                if (gamepad != null)
                    CleanUp();
                gamepad = new EGamepad(1000, 2000);
                gamepad.Initialize();
                SubscribeGamepadEvents();
            }
            catch (Exception)
            {
            }
        }

        public void Connect()
        {
            Initialize();
        }

        public void RegisterButtonClick(GamepadButton button, Action actionDown, string uniqueActionId, string actionName, string actionDescription = "")
        {
            RegisterButtonClick(button, actionDown, null, uniqueActionId, actionName, actionDescription);
        }

        /// <summary>
        /// Registers the action in two steps: the default map takes it unconditionally, and the
        /// current map either updates an action that has the same uniqueActionId or adds the new
        /// action under the button. An actionUp of null means only presses do anything.
        /// </summary>
        public void RegisterButtonClick(GamepadButton button, Action actionDown, Action actionUp, string uniqueActionId, string actionName, string actionDescription = "")
        {
            GamepadAction action = new GamepadAction()
            {
                ActionDown = actionDown,
                ActionUp = actionUp,
                uniqueActionId = uniqueActionId,
                actionName = actionName,
                actionDescription = actionDescription
            };

            //Set default button
            if (!defaultButtonActions.ContainsKey(button))
                defaultButtonActions.TryAdd(button, action);
            else
                defaultButtonActions[button] = action;

            //Set current button action
            var existingAction = currentButtonActions.FirstOrDefault(x => x.Value.uniqueActionId.Equals(uniqueActionId, StringComparison.InvariantCulture)).Value;
            // A registration with no matching id is added. A repeated id updates the stored action
            // in place and keeps its original button key.
            if (existingAction == null)
            {
                // If the button already holds another action, the new action is stored under the
                // button with its type changed to UNBOUND.
                if (!currentButtonActions.TryAdd(button, action))
                {
                    //Button already exists
                    button.ButtonType = GamepadButton.BUTTON_TYPE.UNBOUND;
                    // This changes the ButtonType of the button object that the caller passed in,
                    // and the dictionary key then follows whatever equality GamepadButton defines.
                    // If this second TryAdd also fails, the action is stored only in the defaults.
                    currentButtonActions.TryAdd(button, action);
                }
            }
            else
            {
                //Update existing content
                existingAction.ActionUp = actionUp;
                existingAction.ActionDown = actionDown;
                existingAction.actionName = actionName;
                existingAction.actionDescription = actionDescription;
            }
        }

        /// <summary>
        /// Handlers are detached before the device is disposed and dropped. A later Initialize
        /// therefore attaches to a fresh instance, and no handler stays hooked to the old one.
        /// Connected is reset until the new device reports a connection change.
        /// </summary>
        private void CleanUp()
        {
            Connected = false;
            UnsubscribeGamepadEvents();
            gamepad?.Dispose();
            gamepad = null;
        }

        private void SubscribeGamepadEvents()
        {
            if (gamepad == null)
                return;

            gamepad.OnAnalogUpdated += Gamepad_OnAnalogUpdated;
            gamepad.OnSliderUpdated += Gamepad_OnSliderUpdated;
            gamepad.OnButtonPressed += Gamepad_OnButtonPressed;
            gamepad.OnButtonReleased += Gamepad_OnButtonReleased;
            gamepad.OnGamepadError += Gamepad_OnGamepadError;
            gamepad.OnConnectionChanged += Gamepad_OnConnectionChanged;
        }

        private void UnsubscribeGamepadEvents()
        {
            if (gamepad == null)
                return;

            gamepad.OnAnalogUpdated -= Gamepad_OnAnalogUpdated;
            gamepad.OnSliderUpdated -= Gamepad_OnSliderUpdated;
            gamepad.OnButtonPressed -= Gamepad_OnButtonPressed;
            gamepad.OnButtonReleased -= Gamepad_OnButtonReleased;
            gamepad.OnGamepadError -= Gamepad_OnGamepadError;
            gamepad.OnConnectionChanged -= Gamepad_OnConnectionChanged;
        }

        /// <summary>
        /// Connected changes only through this event or CleanUp. After Initialize it stays false
        /// until the device raises a connection change.
        /// </summary>
        private void Gamepad_OnConnectionChanged(object sender, ConnectionChangedEventArgs args) => Connected = args.Connected;
        /// <summary>
        /// Returns false and 0 when the degree of freedom has no mapping. Otherwise it reads the
        /// mapped field from the analog state. With Surge mapped to X, for example, the result is
        /// state.AxisState.X and the method returns true. An axis type outside the six cases also
        /// returns true, with 0.
        /// </summary>
        protected bool TryGetAxisValue(EJoystick.Gamepad.State_Information.AnalogState state, DegreeOfFreedom DOF, out double axisValue)
        {
            axisValue = 0;
            bool success = currentAxisControls.TryGetValue(DOF, out GamepadAnalogStick.AxisType axisType);

            if (!success)
                return false;

            switch (axisType)
            {
                case GamepadAnalogStick.AxisType.X:
                    axisValue = state.AxisState.X;
                    break;
                case GamepadAnalogStick.AxisType.Y:
                    axisValue = state.AxisState.Y;
                    break;
                case GamepadAnalogStick.AxisType.Z:
                    axisValue = state.AxisState.Z;
                    break;
                case GamepadAnalogStick.AxisType.X_ROTATION:
                    axisValue = state.RotationState.XRotation;
                    break;
                case GamepadAnalogStick.AxisType.Y_ROTATION:
                    axisValue = state.RotationState.YRotation;
                    break;
                case GamepadAnalogStick.AxisType.Z_ROTATION:
                    axisValue = state.RotationState.ZRotation;
                    break;
                default:
                    axisValue = 0;
                    break;
            }

            return success;
        }

        protected abstract void Gamepad_OnAnalogUpdated(object sender, AnalogEventArgs args);
        protected abstract void Gamepad_OnSliderUpdated(object sender, SliderEventArgs args);

        protected abstract void Gamepad_OnButtonPressed(object sender, ButtonPressEventArgs args);

        protected abstract void Gamepad_OnButtonReleased(object sender, ButtonPressEventArgs args);
        /// <summary>
        /// Errors from the device are ignored unless a derived class overrides this method.
        /// </summary>
        protected virtual void Gamepad_OnGamepadError(Exception exception)
        {
        }

        public void Serialize(ESerializer ser)
        {
            SerializeButtonActions(ser);
            SerializeAxisControls(ser);
        }

        private void SerializeButtonActions(ESerializer ser)
        {
        }

        /// <summary>
        /// On save, each entry is written as the degree-of-freedom name and the axis name joined by
        /// "¤", for example "Surge¤X". On load, an empty list keeps the current map. Otherwise the
        /// parsed pairs replace the current map as a whole, and the defaults are left alone.
        /// </summary>
        private void SerializeAxisControls(ESerializer ser)
        {
            List<string> tempList = new List<string>();
            if (ser.IsSaving())
            {
                foreach (var item in currentAxisControls)
                {
                    var DOF = item.Key.ToString();
                    var axis = item.Value.ToString();
                    var listItem = string.Join("¤", DOF, axis);
                    tempList.Add(listItem);
                }

                ser.SerializeStringList(ref tempList, "AxisControls");
            }
            else
            {
                ser.SerializeStringList(ref tempList, "AxisControls");
                if (!tempList.Any())
                    return;

                ConcurrentDictionary<DegreeOfFreedom, GamepadAnalogStick.AxisType> dic = new ConcurrentDictionary<DegreeOfFreedom, GamepadAnalogStick.AxisType>();
                foreach (var item in tempList)
                {
                    var splitItem = item.Split('¤');
                    // A name that does not parse gives the enum's default value. When a degree of
                    // freedom appears twice, TryAdd keeps the first pair.
                    Enum.TryParse(splitItem[0], out DegreeOfFreedom DOF);
                    Enum.TryParse(splitItem[1], out GamepadAnalogStick.AxisType axis);
                    dic.TryAdd(DOF, axis);
                }

                currentAxisControls = new ConcurrentDictionary<DegreeOfFreedom, GamepadAnalogStick.AxisType>(dic);
            }
        }
    }
}
