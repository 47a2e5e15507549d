/*
 * Maps gamepad buttons to registered button actions in two layers, a normal layer and a shift
 * layer, and saves and loads those bindings. Actions are registered through AddDefault, which
 * gives each new action the next integer id and may record a default button for it. BindToAction
 * and ChangeShiftButton then edit the button-to-id dictionaries. At input time GetAction resolves
 * a button through the layer chosen by shiftDown, which FlipShiftState toggles and publishes to
 * the live data handler as "On" or "Off". Serialize stores only the two mappings and the shift
 * button, not the actions themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.ESerializer;
using EJoystick.Gamepad;

namespace NaviModel.ROV_Protocols.Joystick_Information
{
    partial class JoystickButtonHandler : ESerializable
    {
        /// <summary>
        /// Registered actions keyed by id. AddDefault assigns each id as the count at registration,
        /// so registering A and then B gives A id 0 and B id 1.
        /// </summary>
        private Dictionary<int, ButtonAction> actions = new Dictionary<int, ButtonAction>();
        /// <summary>
        /// Normal-layer bindings from (button type, button index) to action id. A button has at
        /// most one action here; BindToAction also moves an action off its previous button, but
        /// AddDefault does not do that.
        /// </summary>
        private Dictionary<(GamepadButton.BUTTON_TYPE, int), int> inputMapping = new Dictionary<(GamepadButton.BUTTON_TYPE, int), int>();
        /// <summary>
        /// Same shape as inputMapping, and read instead of it while shiftDown is true.
        /// </summary>
        private Dictionary<(GamepadButton.BUTTON_TYPE, int), int> inputShiftMapping = new Dictionary<(GamepadButton.BUTTON_TYPE, int), int>();

        /// <summary>
        /// Bindings recorded by AddDefault, which SetToDefault copies back into inputMapping.
        /// </summary>
        private Dictionary<(GamepadButton.BUTTON_TYPE, int), int> defaultMapping = new Dictionary<(GamepadButton.BUTTON_TYPE, int), int>();
        public Dictionary<int, ButtonAction> GetActions {
            get { return actions; }
        }

        /// <summary>
        /// Button that GetAction reports as Action.Shift; null when no shift button is assigned.
        /// </summary>
        private (GamepadButton.BUTTON_TYPE, int)? shiftButton = null;
        private bool shiftDown = false;

        public JoystickButtonHandler()
        {
            // Publishes the initial state, "Off", so the live data shows the shift state before
            // the first flip.
            GlobalSingleton.LiveDataHandler.AddData(GlobalSingleton.DataModel, this.shiftDown ? "On" : "Off", "Shift", "Joystick", null);
        }

        public void FlipShiftState()
        {
            this.shiftDown = !this.shiftDown;
            GlobalSingleton.LiveDataHandler.AddData(GlobalSingleton.DataModel, this.shiftDown ? "On" : "Off", "Shift", "Joystick", null);
        }

        public void AddDefault(ButtonAction action, GamepadButton button = null)
        {
            int actionId;
            // Registering an action equal to one already present reuses its id instead of adding a
            // second entry.
            if (!TryGetActionId(action, out actionId))
            {
                // Using the count as the id keeps ids at 0..n-1 as long as actions are only added
                // here.
                actionId = actions.Count();
                this.actions.Add(actionId, action);
            }

            if (button != null)
            {
                // Replaces any earlier binding of this button in both the live and the default
                // mapping, so the button ends up on this action. Other buttons already bound to
                // the same action keep their binding.
                if (this.inputMapping.ContainsKey((button.ButtonType, button.ButtonIndex)))
                {
                    this.inputMapping.Remove((button.ButtonType, button.ButtonIndex));
                }
                this.inputMapping.Add((button.ButtonType, button.ButtonIndex), actionId);

                if (this.defaultMapping.ContainsKey((button.ButtonType, button.ButtonIndex)))
                {
                    this.defaultMapping.Remove((button.ButtonType, button.ButtonIndex));
                }
                this.defaultMapping.Add((button.ButtonType, button.ButtonIndex), actionId);
            }
        }

        /// <summary>
        /// Linear search by Equals that returns the first matching id; when the action is not
        /// registered it returns false and sets the id to -1.
        /// </summary>
        private bool TryGetActionId(ButtonAction newAction, out int actionId)
        {
            actionId = -1;
            foreach (KeyValuePair<int, ButtonAction> entry in actions)
            {
                if (entry.Value.Equals(newAction))
                {
                    actionId = entry.Key;
                    return true;
                }
            }
            return false;
        }

        public bool BindToAction(int actionId, GamepadButton button = null, bool shift = false)
        {
            if (!this.actions.ContainsKey(actionId))
            {
                return false;

            }
            // A null button unbinds the action by removing the first normal-layer entry that
            // points at it, whatever shift says. Returning right after Remove ends the loop before
            // the dictionary is enumerated again.
            if (button == null)
            {
                foreach (var keyValuePair in this.inputMapping)
                {
                    int value = keyValuePair.Value;
                    if (actionId == value)
                    {
                        this.inputMapping.Remove(keyValuePair.Key);
                        return true;
                    }

                }
                return false;
            }

            (GamepadButton.BUTTON_TYPE, int) buttonTuple = (button.ButtonType, button.ButtonIndex);
            // Binding the shift button to an action takes away its shift role, because GetAction
            // checks the shift button first and would otherwise never reach the new binding.
            if (this.shiftButton == buttonTuple)
            {
                this.shiftButton = null;
            }

            if (!shift)
            {
                // If the button already holds this action, nothing changes. Otherwise the button's
                // old action is dropped: for example, a button with index 3 bound to id 1 and
                // rebound to id 2 leaves id 1 unbound.
                if (this.inputMapping.ContainsKey(buttonTuple))
                {
                    if (this.inputMapping[buttonTuple] == actionId)
                    {
                        return true;
                    }
                    this.inputMapping.Remove(buttonTuple);
                }

                // The binding moves rather than copies: the button that held this action loses it,
                // so GetButtonString shows one button for the action.
                if (this.inputMapping.ContainsValue(actionId))
                {
                    var item = this.inputMapping.First(x => x.Value == actionId);
                    var key = item.Key;
                    this.inputMapping.Remove(key);
                }

                this.inputMapping.Add(buttonTuple, actionId);
                return true;
            }

            // Same steps as the normal layer, applied only to the shift layer.
            if (this.inputShiftMapping.ContainsKey(buttonTuple))
            {
                if (this.inputShiftMapping[buttonTuple] == actionId)
                {
                    return true;
                }
                this.inputShiftMapping.Remove(buttonTuple);
            }

            if (this.inputShiftMapping.ContainsValue(actionId))
            {
                var item = this.inputShiftMapping.First(x => x.Value == actionId);
                var key = item.Key;
                this.inputShiftMapping.Remove(key);
            }

            this.inputShiftMapping.Add(buttonTuple, actionId);
            return true;
        }

        public bool ChangeShiftButton(GamepadButton button)
        {
            if (button == null)
            {
                return false;
            }

            (GamepadButton.BUTTON_TYPE, int) buttonTuple = (button.ButtonType, button.ButtonIndex);
            if (this.shiftButton == buttonTuple)
            {
                return true;
            }

            // The new shift button is removed from both layers so it no longer also carries an
            // action binding.
            if (this.inputMapping.ContainsKey(buttonTuple))
            {
                this.inputMapping.Remove(buttonTuple);
            }

            if (this.inputShiftMapping.ContainsKey(buttonTuple))
            {
                this.inputShiftMapping.Remove(buttonTuple);
            }

            this.shiftButton = buttonTuple;

            return true;
        }

        public Action GetAction(GamepadButton button)
        {
            (GamepadButton.BUTTON_TYPE, int) buttonTuple = (button.ButtonType, button.ButtonIndex);

            // Expects a non-null button. The shift button is checked first, so it reports
            // Action.Shift whether or not shift is down.
            if (this.shiftButton == buttonTuple)
            {
                return Action.Shift;
            }

            // While shift is down only the shift layer is read. A button bound only in the normal
            // layer then gives Action.Unknown rather than its normal action.
            if (this.shiftDown)
            {
                if (this.inputShiftMapping.ContainsKey(buttonTuple))
                {
                    return this.actions[this.inputShiftMapping[buttonTuple]].Action;
                }
            }
            else
            {
                if (this.inputMapping.ContainsKey(buttonTuple))
                {
                    return this.actions[this.inputMapping[buttonTuple]].Action;
                }
            }

            return Action.Unknown;
        }

        /// <summary>
        /// Returns the button bound to action id i in the chosen layer as the tuple's text, "(type,
        /// index)", or "Unbound". If several buttons share the action, the first one enumerated is
        /// used.
        /// </summary>
        public string GetButtonString(int i, bool shift = false)
        {
            if (!shift)
            {
                if (this.inputMapping.ContainsValue(i))
                {
                    return this.inputMapping.FirstOrDefault(x => x.Value == i).Key.ToString();
                }
                return "Unbound";
            }
            if (this.inputShiftMapping.ContainsValue(i))
            {
                return this.inputShiftMapping.FirstOrDefault(x => x.Value == i).Key.ToString();
            }
            return "Unbound";
        }

        public string GetShiftButton()
        {
            if (!this.shiftButton.HasValue)
            {
                return "Unbound";
            }

            // Nullable ToString gives the underlying tuple's text, in the same "(type, index)"
            // form as GetButtonString.
            return this.shiftButton.ToString();
        }

        public void SetToDefault()
        {
            // Copied so that later bindings change inputMapping without altering the defaults.
            // shiftDown is left as it is.
            this.inputMapping = new Dictionary<ValueTuple<GamepadButton.BUTTON_TYPE, int>, int>(this.defaultMapping);
            this.inputShiftMapping = new Dictionary<(GamepadButton.BUTTON_TYPE, int), int>();
            this.shiftButton = null;
        }

        /// <summary>
        /// No list members to serialize.
        /// </summary>
        public void SerializeList(string sListName, System.Collections.Generic.List<ESerializable> v, bool bSaving)
        {
        }

        public void Serialize(ESerializer ser)
        {
            // Written and read in this order, each under its own key: normal mappings, shift
            // mappings, then the shift button.
            SerializeInputMapping(ser);
            SerializeInputShiftMapping(ser);
            SerializeShiftButton(ser);
        }

        /// <summary>
        /// Saves or loads inputMapping as strings of the form "type,index¤actionId". Loading
        /// replaces the whole dictionary. Ids are stored only as numbers, so they resolve in
        /// actions only when the same actions were registered with AddDefault in the same order.
        /// </summary>
        private void SerializeInputMapping(ESerializer ser)
        {
            var mappingString = new List<string>();
            if (ser.IsSaving())
            {
                foreach (KeyValuePair<ValueTuple<GamepadButton.BUTTON_TYPE, int>, int> kvp in this.inputMapping)
                {
                    var (type, index) = kvp.Key;
                    int act = kvp.Value;
                    var btnTypeStr = type.ToString();
                    var btnIndexStr = index.ToString();
                    var actStr = act.ToString();

                    // For example, button index 3 bound to id 5 gives "<type>,3¤5".
                    string ms = $"{btnTypeStr},{btnIndexStr}¤{actStr}";

                    mappingString.Add(ms);
                }

                ser.SerializeStringList(ref mappingString, "Input_Mappings");
            }
            else
            {
                ser.SerializeStringList(ref mappingString, "Input_Mappings");

                var mapping = new Dictionary<(GamepadButton.BUTTON_TYPE, int), int>();
                foreach (var ms in mappingString)
                {
                    // Each entry needs both separators, or k[1] or v[1] is out of range. Failed
                    // parses are ignored and leave 0 or the enum's default value, and two entries
                    // for the same button make Add throw.
                    var v = ms.Split('¤');
                    var k = v[0].Split(',');
                    GamepadButton.BUTTON_TYPE type;
                    _ = Enum.TryParse<GamepadButton.BUTTON_TYPE>(k[0], out type);
                    _ = int.TryParse(k[1], out int index);
                    _ = int.TryParse(v[1], out int action);
                    mapping.Add((type, index), action);
                }
                this.inputMapping = new Dictionary<ValueTuple<GamepadButton.BUTTON_TYPE, int>, int>(mapping);
            }
        }

        /// <summary>
        /// Same format and load rules as SerializeInputMapping, applied to the shift layer under
        /// "Shift_Input_Mappings".
        /// </summary>
        private void SerializeInputShiftMapping(ESerializer ser)
        {
            var mappingString = new List<string>();
            if (ser.IsSaving())
            {
                foreach (KeyValuePair<ValueTuple<GamepadButton.BUTTON_TYPE, int>, int> kvp in this.inputShiftMapping)
                {
                    var (type, index) = kvp.Key;
                    int act = kvp.Value;
                    var btnTypeStr = type.ToString();
                    var btnIndexStr = index.ToString();
                    var actStr = act.ToString();

                    string ms = $"{btnTypeStr},{btnIndexStr}¤{actStr}";

                    mappingString.Add(ms);
                }

                ser.SerializeStringList(ref mappingString, "Shift_Input_Mappings");
            }
            else
            {
                ser.SerializeStringList(ref mappingString, "Shift_Input_Mappings");

                var mapping = new Dictionary<(GamepadButton.BUTTON_TYPE, int), int>();
                foreach (var ms in mappingString)
                {
                    var v = ms.Split('¤');
                    var k = v[0].Split(',');
                    GamepadButton.BUTTON_TYPE type;
                    _ = Enum.TryParse<GamepadButton.BUTTON_TYPE>(k[0], out type);
                    _ = int.TryParse(k[1], out int index);
                    _ = int.TryParse(v[1], out int action);
                    mapping.Add((type, index), action);
                }
                this.inputShiftMapping = new Dictionary<ValueTuple<GamepadButton.BUTTON_TYPE, int>, int>(mapping);
            }
        }

        private void SerializeShiftButton(ESerializer ser)
        {
            var shiftBtnString = string.Empty;
            if (ser.IsSaving())
            {
                string typeStr;
                string indexStr;
                if (this.shiftButton != null)
                {
                    typeStr = this.shiftButton.Value.Item1.ToString();
                    indexStr = this.shiftButton.Value.Item2.ToString();
                }
                else
                {
                    // An unassigned shift button is written as "unbound¤unbound"; loading checks
                    // only the first part for that marker.
                    typeStr = "unbound";
                    indexStr = "unbound";
                }
                shiftBtnString = $"{typeStr}¤{indexStr}";
                ser.SerializeString(ref shiftBtnString, "Shift_Button");
            }
            else
            {
                ser.SerializeString(ref shiftBtnString, "Shift_Button");
                var s = shiftBtnString.Split('¤');
                if (s[0] == "unbound")
                {
                    this.shiftButton = null;
                    return;
                }

                // Failed parses are ignored and give the enum's default value and index 0.
                _ = Enum.TryParse(s[0], out GamepadButton.BUTTON_TYPE type);
                _ = int.TryParse(s[1], out int index);
                this.shiftButton = (type, index);
            }

        }

        public string GetTypeName()
        {
            return "JoystickButtonHandler";
        }
    }
}
