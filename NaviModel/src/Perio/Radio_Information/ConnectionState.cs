/*
 * Radio connection states, each with a display text through FriendlyName, with NotChecked as a
 * third value beside Connected and Disconnected.
 */
using static Alvetro.Utils.Extensions;

namespace NaviModel.Perio.Radio_Information
{
    public enum ConnectionState
    {
        [FriendlyName("Connected")]
        Connected,
        [FriendlyName("Disconnected")]
        Disconnected,
        [FriendlyName("Not checked")]
        NotChecked
    }
}
