/*
 * Status event adding the time reconnecting began; DateTime.MinValue means it was never set.
 */
using System;

namespace NaviModel.Perio.Network_communication.Connection_Events
{

    internal class ReconnectionStatusEvent : ConnectionStatusEvent
    {
        public DateTime ReconnectingSince { get; set; } = DateTime.MinValue;
    }
}
