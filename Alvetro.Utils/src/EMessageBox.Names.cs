namespace Alvetro.Utils
{
    // Names the program uses with EMessageBox: button sets (the "|"-separated texts Show takes) and answers.
    public partial class EMessageBox
    {
        public static class Buttons
        {
            public const string OK = "OK";
        }

        /// <summary>The index Show returns for the first button (OK of "OK|Cancel").</summary>
        public enum Result { Ok = 0 }

        public EMessageBox(string message, string caption, string buttons) : this(message, caption, buttons, MessageIcon.auto) { }

        public static void ShowError(string text) => ShowError(text, "Error");
    }
}
