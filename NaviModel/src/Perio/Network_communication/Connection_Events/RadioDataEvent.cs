/*
 * Connection event wrapping a raw byte payload, which is null until assigned.
 */
namespace NaviModel.Perio.Network_communication.Connection_Events
{
    internal class RadioDataEvent : BaseConnectionEvent
    {
        public byte[] Data { get; set; }
    }
}
