/*
 * Instrument connection states numbered 0 to 3 from Disconnected, plus delegate types that pass a
 * ConnectionState or a pipeline string to handlers.
 */
namespace NaviModel.Photogrammetry.Instruments
{
    public enum ConnectionState
    {
        Disconnected,
        Connected,
        TestingConnection,
        BandwidthLimitations
    }
    public delegate void ConnectionChangeEventHandler(ConnectionState connectionState);
    public delegate void PipelineEventHandler(string pipeline);
}
