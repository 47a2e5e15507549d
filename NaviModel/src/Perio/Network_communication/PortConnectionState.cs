/*
 * Port link states Connected (0), Disconnected (1) and Reconnecting (2).
 */
namespace NaviModel.Perio.Network_communication
{
    public enum PortConnectionState
    {
        Connected,
        Disconnected,
        Reconnecting
    }
}
