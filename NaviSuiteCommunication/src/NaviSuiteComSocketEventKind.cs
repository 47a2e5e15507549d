/*
 * Names the kinds of socket event: connecting, errors, disconnecting and message traffic.
 */
namespace NaviSuiteCommunication
{
    public enum NaviSuiteComSocketEventKind
    {
        Unknown,
        TryConnect,
        Connected,
        ConnectionError,
        Disconnected,
        IncomingMessage,
        OutgoingMessage,
        /// <summary>
        /// Count comes last, so its value, 7, equals the number of kinds declared before it.
        /// </summary>
        Count
    }
}
