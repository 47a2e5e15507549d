/*
 * Frame types with display labels, and a selector that is initialized with a frame type and
 * reports the current one.
 */
namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information
{
    /// <summary>
    /// Standard is 0 and so the default value; None is last at 3.
    /// </summary>
    public enum FrameType { [Alvetro.Utils.Extensions.FriendlyName("Standard")] Standard, [Alvetro.Utils.Extensions.FriendlyName("Heavy")] Heavy, [Alvetro.Utils.Extensions.FriendlyName("Custom")] Custom, [Alvetro.Utils.Extensions.FriendlyName("None")] None };

    interface IFrameSelector
    {
        void Initialize(FrameType newFrame);
        FrameType Current();
    }
}
