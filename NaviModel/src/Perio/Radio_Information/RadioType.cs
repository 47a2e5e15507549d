/*
 * Radio roles Transceiver (0) and Receiver (1), each with a display text through FriendlyName.
 */
using static Alvetro.Utils.Extensions;

namespace NaviModel.Perio.Radio_Information
{
    public enum RadioType
    {
        [FriendlyName("Transceiver")]
        Transceiver,
        [FriendlyName("Receiver")]
        Receiver
    }
}
