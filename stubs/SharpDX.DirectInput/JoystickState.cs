// Stands for SharpDX.DirectInput.JoystickState, JoystickUpdate, JoystickOffset and ResultCode:
// the DIJOYSTATE layout (six axes, two sliders, four hats, 32 buttons) and its error codes.
namespace SharpDX.DirectInput
{
    public enum JoystickOffset
    {
        X = 0, Y = 4, Z = 8, RotationX = 12, RotationY = 16, RotationZ = 20, Sliders0 = 24, Sliders1 = 28,
        PointOfViewControllers0 = 32, PointOfViewControllers1 = 36, PointOfViewControllers2 = 40, PointOfViewControllers3 = 44,
        Buttons0 = 48, Buttons1, Buttons2, Buttons3, Buttons4, Buttons5, Buttons6, Buttons7,
        Buttons8, Buttons9, Buttons10, Buttons11, Buttons12, Buttons13, Buttons14, Buttons15,
        Buttons16, Buttons17, Buttons18, Buttons19, Buttons20, Buttons21, Buttons22, Buttons23,
        Buttons24, Buttons25, Buttons26, Buttons27, Buttons28, Buttons29, Buttons30, Buttons31,
    }

    public struct JoystickUpdate
    {
        public JoystickOffset Offset;
        public int Value;
        public int Timestamp;
        public int Sequence;

        public override string ToString() => string.Format("Offset: {0}, Value: {1} Timestamp: {2} Sequence: {3}", Offset, Value, Timestamp, Sequence);
    }

    public class JoystickState
    {
        public int X, Y, Z, RotationX, RotationY, RotationZ;
        public int[] Sliders = new int[2];
        public int[] PointOfViewControllers = new int[4];
        /// <summary>
        /// Only 32 buttons are kept. SharpDX's JoystickState follows DIJOYSTATE2, with 128 buttons
        /// plus velocity, acceleration and force fields, so those members exist only in the
        /// library.
        /// </summary>
        public bool[] Buttons = new bool[32];

        internal int Get(JoystickOffset offset)
        {
            switch (offset)
            {
                case JoystickOffset.X: return X;
                case JoystickOffset.Y: return Y;
                case JoystickOffset.Z: return Z;
                case JoystickOffset.RotationX: return RotationX;
                case JoystickOffset.RotationY: return RotationY;
                case JoystickOffset.RotationZ: return RotationZ;
                case JoystickOffset.Sliders0: return Sliders[0];
                case JoystickOffset.Sliders1: return Sliders[1];
            }
            if (offset < JoystickOffset.Buttons0)
                return PointOfViewControllers[(offset - JoystickOffset.PointOfViewControllers0) / 4];
            return Buttons[offset - JoystickOffset.Buttons0] ? 128 : 0;
        }

        internal void Set(JoystickOffset offset, int value)
        {
            switch (offset)
            {
                case JoystickOffset.X: X = value; return;
                case JoystickOffset.Y: Y = value; return;
                case JoystickOffset.Z: Z = value; return;
                case JoystickOffset.RotationX: RotationX = value; return;
                case JoystickOffset.RotationY: RotationY = value; return;
                case JoystickOffset.RotationZ: RotationZ = value; return;
                case JoystickOffset.Sliders0: Sliders[0] = value; return;
                case JoystickOffset.Sliders1: Sliders[1] = value; return;
            }
            if (offset < JoystickOffset.Buttons0)
                PointOfViewControllers[(offset - JoystickOffset.PointOfViewControllers0) / 4] = value;
            else
                Buttons[offset - JoystickOffset.Buttons0] = value != 0;
        }
    }

    /// <summary>
    /// Only these two codes are declared. SharpDX's ResultCode has many more DirectInput results.
    /// </summary>
    public static class ResultCode
    {
        public static readonly ResultDescriptor InputLost = new ResultDescriptor(unchecked((int)0x8007001E), "SharpDX.DirectInput", "DIERR_INPUTLOST", "InputLost");
        public static readonly ResultDescriptor NotAcquired = new ResultDescriptor(unchecked((int)0x8007000C), "SharpDX.DirectInput", "DIERR_NOTACQUIRED", "NotAcquired");
    }
}
