using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>The mouse buttons' state right now (drag loops that must stop when the button is let go).</summary>
    public static class Mouse
    {
        public static bool leftIsCurrentlyDown()
        {
            return (Control.MouseButtons & MouseButtons.Left) != 0;
        }

        public static bool rightIsCurrentlyDown()
        {
            return (Control.MouseButtons & MouseButtons.Right) != 0;
        }
    }
}
