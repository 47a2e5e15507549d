/*
 * Identifies one control by its type and index, with value equality and hashing, so buttons can
 * key lookups and compare equal across separately created instances.
 */
namespace EJoystick.Gamepad
{
    public class GamepadButton
    {
        
        public enum BUTTON_TYPE
        {
            BUTTON,
            DPAD,
            UNBOUND,
            // Named by the main program's button registrations; appended so stored values keep theirs.
            SHOULDER
        }

        public int ButtonIndex;
        public BUTTON_TYPE ButtonType;
        public string ButtonName
        {
            get
            {
                // Bound buttons read like "BUTTON_5" or "DPAD_2", while any UNBOUND button reads
                // "Unbound" whatever its index.
                if (ButtonType != BUTTON_TYPE.UNBOUND) return ButtonType.ToString() + "_" + ButtonIndex.ToString();
                return "Unbound";
            }
        }

        public GamepadButton(BUTTON_TYPE buttonType, int buttonIndex)
        {
            this.ButtonType = buttonType;
            this.ButtonIndex = buttonIndex;
        }
        public override int GetHashCode()
        {
            // Type scaled by 100000 plus index keeps hashes distinct for indexes below 100000,
            // e.g. DPAD (1) index 3 gives 100003.
            return ((int)ButtonType * 100000) + ButtonIndex;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GamepadButton);
        }

        public bool Equals(GamepadButton button)
        {
            if (button == null) return false;
            return (ButtonType == button.ButtonType &&  ButtonIndex == button.ButtonIndex);
        }

        public override string ToString()
        {
            // This form uses a space, e.g. "DPAD 3", unlike ButtonName.
            return string.Format("{0} {1}", ButtonType, ButtonIndex);
        }
    }
}
