/*
 * Empty abstract base for events passed to connection data callbacks.
 */
namespace NaviModel.Perio.Network_communication.Connection_Events
{
    internal abstract class BaseConnectionEvent
    {
    }
}
