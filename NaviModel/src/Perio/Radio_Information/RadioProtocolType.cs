/*
 * Ways a radio can be reached, TCP, Serial or Simulator, each paired with a display text.
 */
using static Alvetro.Utils.Extensions;

namespace NaviModel.Perio.Radio_Information
{
    public enum RadioProtocolType
    {
        [FriendlyName("TCP")]
        TCP,
        [FriendlyName("Serial")]
        Serial,
        [FriendlyName("Simulator")]
        Simulator
    }
}
