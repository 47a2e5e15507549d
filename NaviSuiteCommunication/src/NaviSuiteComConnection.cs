using System;

namespace NaviSuiteCommunication
{
    /// <summary>
    /// The TCP link to the navigation suite: one NaviSuiteComSocket reading PACKET_SIZE frames,
    /// whose events are passed to the NaviSuitEventHandler events.
    /// </summary>
    public class NaviSuiteComConnection : NaviSuitEventHandler
    {
        private NaviSuiteComSocket socket;

        /// <summary>
        /// Starts connecting; the outcome arrives on ConnectionStateChange. Exceptions thrown by
        /// event handlers go to user_exception_callback.
        /// </summary>
        public void Connect(string host_or_ip, int port, Action<Exception> user_exception_callback = null)
        {
            usercode_exception_callback = user_exception_callback;
            socket = new NaviSuiteComSocket(OnSocketEvent, host_or_ip, port, HKInterf.PACKET_SIZE, HKInterf.PacketBytesToRead);
        }

        public void Send(byte[] raw_msg)
        {
            socket.EnqueueSendEvent(raw_msg);
        }

        public void Disconnect()
        {
            socket?.Disconnect();
        }

        private void OnSocketEvent(NaviSuiteComSocketEventArgs ea)
        {
            switch (ea.kind)
            {
                case NaviSuiteComSocketEventKind.IncomingMessage:
                    OnIncomingMessage(ea);
                    break;
                case NaviSuiteComSocketEventKind.OutgoingMessage:
                    OnOutgoingMessage(ea);
                    break;
                default:
                    OnConnectionStateChange(ea);
                    break;
            }
        }
    }
}
