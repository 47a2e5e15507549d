/*
 * Connection event holding an EventType state, which stays Unknown until a caller assigns it.
 */
namespace NaviModel.Perio.Network_communication.Connection_Events
{
    internal class ConnectionStatusEvent : BaseConnectionEvent
    {
        public EventType Event { get; set; } = EventType.Unknown;

        public enum EventType
        {
            Unknown,
            Connected,
            Disconnected,
            Reconnecting
        };
    }
}
