using SelroNor;

namespace NaviModel
{
    /// <summary>
    /// The pilot's screen that the ROV mission's instruments open their settings dialogs on: the
    /// look those dialogs share (like PropertyForm.skin for property views).
    /// </summary>
    public static class VirtualScreen
    {
        public static AutoControl.ACSkin skin = new AutoControl.ACSkin("VirtualScreen");
    }
}
